/*
 * Kinds of device app; a device's Microscope app is preferred when selecting it.
 */
namespace EVTARA.FIT.FiberChek.Mobile
{
    public enum DeviceAppType
    {
        Microscope,
        OPM,
        Import
    }
}
