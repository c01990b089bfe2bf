/*
 * UpdateFirmware returns NoUpgrade without touching the device. None of the three events is raised
 * anywhere in this class, and OnDevIntReconnected has an empty body.
 */
using System;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;


namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Controls the firmware update process. 
    /// </summary>
    public class OPMFirmwareUpdater
    {
        public static void OnDevIntReconnected()
        {
        }

        public static event Action<ManualResetEvent> FirmwareUpdateStarted;
        public static event Action FirmwareBootComplete;
        public static event Action<OPMFirmwareResult> FirmwareUpdateComplete;
        public static bool CancelUpdate { get; set; }

        public static OPMFirmwareResult UpdateFirmware(OPMDeviceHost _device)
        {
            return OPMFirmwareResult.NoUpgrade;
        }
    }
}
