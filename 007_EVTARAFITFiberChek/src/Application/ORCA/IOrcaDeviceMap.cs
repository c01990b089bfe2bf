namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Interface for an object that maps physical ORCA devices to their logical devices.
    /// </summary>
    public interface IOrcaDeviceMap
    {
        IOrcaDevice TryFindPhysicalDevice(object logicalDevice);

        object[] TryFindLogicalDevices(IOrcaDevice physicalDevice);
    }
}
