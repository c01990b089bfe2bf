/*
 * Reports whether an IOPMDevice supports import, which is true only for the ELBCP, PortMaster and
 * NETAA device types.
 */
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public static class OPMDeviceExtensions
    {
        public static bool SupportsImport(this IOPMDevice device)
        {
            return device.DeviceType == DeviceType.ELBCP ||
                   device.DeviceType == DeviceType.PortMaster ||
                   device.DeviceType == DeviceType.NETAA;
        }
    }
}
