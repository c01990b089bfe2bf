using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Discovery of the microscopes (models over their device hosts) as they arrive and leave.
    /// </summary>
    public interface IMicroscopeDeviceDiscovery : IDiscovery<MicroscopeBase>
    {
    }
}
