/*
 * Edits a copy of an OPM device's stored wavelengths and writes the differences back on commit.
 * The constructor clones every entry of the device's list into an observable collection, so edits
 * reach the device only through CommitChanges. ValidateInputs rejects an empty list and any count
 * above the device maximum. CommitChanges compares both lists by wavelength, then removes, adds
 * and updates entries on the device, and logs a warning if the device's list afterwards differs
 * from the edited one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class StoredWavelengthsSetup : SetupGroup, IValidateInputs
    {
        private IOPMDevice _device;

        private IMessageBoxService _msgBoxSvc;

        public StoredWavelengthsSetup(
            IOPMDevice device,
            IEventScope eventScope,
            ILoggerFactory loggerFactory,
            IMessageBoxService msgBoxSvc)
            : base((LocalizedString)"OPM Stored Wavelengths",
            eventScope,
            loggerFactory,
            EventIDs.Window.DeviceSetupPreviewClosed.FullName(),
            EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _device = device;
            DefaultWavelengths = OPMDeviceHost.DefaultWavelengths;

            // Cloning keeps the user's edits from changing the device's own entries, so
            // CommitChanges can still diff against the unedited values.
            StoredWavelengths = new ObservableCollection<StoredWavelength>((from w in _device.StoredWavelengthInfo select w.Clone()));
            _msgBoxSvc = msgBoxSvc;
        }

        public ObservableCollection<StoredWavelength> StoredWavelengths
        {
            get;
            private set;
        }

        public ReadOnlyCollection<int> DefaultWavelengths
        {
            get;
            private set;
        }

        public override void CommitChanges()
        {
            // Determine what stored wavelengths were added, what stored wavelengths are new,
            // and how many wavelengths were removed.
            var updatedWavelengthsDict = StoredWavelengths.ToDictionary((StoredWavelength w) => { return w.Wavelength; });
            var initSWDict = _device.StoredWavelengthInfo.ToDictionary((StoredWavelength w) => { return w.Wavelength; });

            // Example: device holds 1310 and 1550, edited list holds 1550 with changes and 1625;
            // added is [1625], removed is [1310], common is [1550].
            var addedWavelengths = updatedWavelengthsDict.Keys.Except(initSWDict.Keys).ToArray();
            var removedWavelengths = initSWDict.Keys.Except(updatedWavelengthsDict.Keys).ToArray();
            var commonWavelengths = initSWDict.Keys.Intersect(updatedWavelengthsDict.Keys).ToArray();

            List<int> updatedWavelengths = new List<int>();
            foreach (var wavelength in commonWavelengths)
            {
                // A common wavelength counts as updated only when StoredWavelength.Equals reports
                // the edited entry differs from the device's entry.
                if (!updatedWavelengthsDict[wavelength].Equals(initSWDict[wavelength]))
                {
                    updatedWavelengths.Add(wavelength);
                }
            }

            Logger.Debug("User added: " + string.Join(", ", addedWavelengths.Select(i => i.ToString()).ToArray()));
            Logger.Debug("User removed: " + string.Join(", ", removedWavelengths.Select(i => i.ToString()).ToArray()));
            Logger.Debug("User updated: " + string.Join(", ", updatedWavelengths.Select(i => i.ToString()).ToArray()));

            // Remove user-selected wavelengths
            _device.RemoveStoredWavelengths.ExecuteNow(removedWavelengths);

            // Additions are sent as wavelength numbers only; their full entries follow in the
            // update call below, together with the changed ones.
            _device.AddStoredWavelengths.ExecuteNow(addedWavelengths);

            // Update all new and updated wavelengths
            var updateWLengthInfos = new List<StoredWavelength>();
            foreach (var wLength in addedWavelengths.Concat(updatedWavelengths))
            {
                updateWLengthInfos.Add(updatedWavelengthsDict[wLength]);
            }

            _device.UpdateWavelengthInfo.ExecuteNow(updateWLengthInfos);

            // The device list is read again after the three commands and both lists are sorted by
            // wavelength before comparing.
            var orig = _device.StoredWavelengthInfo.OrderBy((StoredWavelength w) => { return w.Wavelength; }).ToArray();
            var upd = StoredWavelengths.OrderBy((StoredWavelength w) => { return w.Wavelength; }).ToArray();

            bool sizesMatch = orig.Length == upd.Length;
            if (!sizesMatch)
            {
                Logger.Warn("Counts are not equal.");
            }

            // Item comparison runs only when counts match; mismatches are logged as warnings and
            // not raised or rolled back.
            if (sizesMatch && !orig.SequenceEqual(upd))
            {
                Logger.Warn("Items are not equal.");
            }

        }

        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;

        /// <summary>
        /// An empty list fails with ZeroStoredWavelengthsError; a count above the device maximum
        /// fails with a message that includes that maximum, e.g. 9 entries with a maximum of 8.
        /// Exactly the maximum passes, and false is returned even when no handler is attached.
        /// </summary>
        public bool ValidateInputs()
        {
            bool success = true;
            if (this.StoredWavelengths.Count == 0)
            {
                string msg = "ZeroStoredWavelengthsError".Localize();
                success = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("StoredWavelengths.Count", msg));
                }
            }
            else if (this.StoredWavelengths.Count > _device.MaxAllowableStoredWavelengths)
            {
                success = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs(
                        "StoredWavelengths.Count",
                        "MaxStoredWavelengthError".Localize().FormatAux(_device.MaxAllowableStoredWavelengths)));
                }
            }

            return success;
        }
    }
}
