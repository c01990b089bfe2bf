using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Discovery of the power meter device hosts.
    /// </summary>
    public interface IOPMDevHostDiscovery : IDiscovery<OPMDeviceHost>
    {
    }
}
