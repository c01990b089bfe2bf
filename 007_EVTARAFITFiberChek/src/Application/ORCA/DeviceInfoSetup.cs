/*
 * Shows identity and battery data read from a microscope, handset or adapter object. Load copies
 * values from whichever of these types the object is, on a thread-pool thread, and then raises a
 * change notice for each property it copies. Repeated Load calls while loading or after loading do
 * nothing. Nothing here is edited, so committing does nothing.
 */
using System;
using System.Threading;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// The device information page of an SCF device (microscope, handset or Wi-Fi adapter): its serial number
    /// (the printed label), device ID, hardware and firmware versions and, for battery devices, the battery.
    /// Read from the device on load, off the caller's thread.
    /// </summary>
    public class DeviceInfoSetup : SetupGroup
    {
        private object _device;

        public DeviceInfoSetup(object device, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base((LocalizedString)"Device Information", eventScope, loggerFactory, MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _device = device;
            // Both flags come from the same test, so they are true for exactly the same devices:
            // handsets and adapters.
            SupportsBatteryInfo = SupportsBatteryStatus = device is IOrcaDevice || device is IPacuDevice;
        }

        public string SerialNumber { get; private set; }
        public string DeviceID { get; private set; }
        public string HardwareVersion { get; private set; }
        public Version FirmwareVersion { get; private set; }
        public int? BatteryLevelPercent { get; private set; }
        public double? BatteryLevelVolts { get; private set; }
        public BatteryStatus? BatteryStatus { get; private set; }
        public bool SupportsBatteryInfo { get; private set; }
        public bool SupportsBatteryStatus { get; private set; }

        public override void Load()
        {
            if (IsLoaded || IsLoading)
            {
                return;
            }
            // Set before the work is queued, so a second Load right after this one returns at the
            // guard.
            IsLoading = true;
            ThreadPool.QueueUserWorkItem(o =>
            {
                DoLoad();
                // Notices are raised from the pool thread, and only after every value has been
                // set.
                foreach (var name in new[] { "SerialNumber", "DeviceID", "HardwareVersion", "FirmwareVersion", "BatteryLevelPercent", "BatteryLevelVolts", "BatteryStatus" })
                {
                    NotifyPropertyChanged(name);
                }
                IsLoading = false;
                // IsLoaded is set last, so a Load arriving in between still sees IsLoading and
                // returns.
                IsLoaded = true;
            });
        }

        private void DoLoad()
        {
            // The microscope test comes first, so an object that matches more than one type is
            // read as a microscope.
            var microscope = _device as SCFMicroscope;
            var orca = _device as IOrcaDevice;
            var pacu = _device as IPacuDevice;
            if (microscope != null)
            {
                // The device's own SerialNumber is shown as DeviceID.
                SerialNumber = microscope.Label;
                DeviceID = microscope.SerialNumber;
                HardwareVersion = microscope.HardwareVersion;
                FirmwareVersion = microscope.FirmwareVersion;
            }
            else if (orca != null)
            {
                SerialNumber = orca.Label;
                DeviceID = orca.SerialNumber;
                HardwareVersion = orca.DeviceHardwareVersion;
                FirmwareVersion = orca.DeviceFirmwareVersion;
                BatteryLevelPercent = orca.BatteryLevelPercent;
                BatteryLevelVolts = orca.BatteryLevelVolts;
                BatteryStatus = orca.BatteryStatus;
            }
            else if (pacu != null)
            {
                SerialNumber = pacu.Label;
                DeviceID = pacu.SerialNumber;
                HardwareVersion = pacu.HardwareVersion;
                FirmwareVersion = pacu.CurrentFirmwareVersion;
                // A negative level means unknown and becomes null: 57 stays 57, and -1 becomes
                // null.
                BatteryLevelPercent = pacu.BatteryLevel >= 0 ? pacu.BatteryLevel : (int?)null;
                BatteryLevelVolts = pacu.BatteryLevelVolts;
                BatteryStatus = pacu.BatteryStatus;
            }
        }

        /// <summary>
        /// Empty because the page has nothing to write back.
        /// </summary>
        public override void CommitChanges()
        {
        }
    }
}
