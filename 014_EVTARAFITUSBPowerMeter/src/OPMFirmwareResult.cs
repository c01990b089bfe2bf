using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Used to describe the status of the a possible firmware update.
    /// </summary>
    public enum OPMFirmwareResult
    {
        Success,
        FirmwareLoadFailed,
        UnableToInitializeDFU,
        EraseFlashError,
        FlashDeviceError,
        CreateHexFile,
        Canceled,
        NoUpgrade,
        CannotUpgradeOverBluetooth
    }
}
