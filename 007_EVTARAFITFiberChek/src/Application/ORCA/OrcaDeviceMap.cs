/*
 * Looks up a handset by reference to its logical microscope or OPM, and lists a handset's logical
 * devices, microscope first, leaving out any that are not set.
 */
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Maps the handsets of the device manager to their logical microscope and OPM, and back.
    /// </summary>
    public class OrcaDeviceMap : IOrcaDeviceMap
    {
        private IOrcaDeviceManager _deviceMgr;

        public OrcaDeviceMap(IOrcaDeviceManager deviceMgr)
        {
            _deviceMgr = deviceMgr;
        }

        public IOrcaDevice TryFindPhysicalDevice(object logicalDevice)
        {
            // Without this check, null would match any handset that lacks a microscope or an OPM.
            if (logicalDevice == null)
            {
                return null;
            }
            return _deviceMgr.AvailableDevices.FirstOrDefault(d => d.LogicalPCM == logicalDevice || d.LogicalOPM == logicalDevice);
        }

        public object[] TryFindLogicalDevices(IOrcaDevice physicalDevice)
        {
            return new object[] { physicalDevice.LogicalPCM, physicalDevice.LogicalOPM }.Where(d => d != null).ToArray();
        }
    }
}
