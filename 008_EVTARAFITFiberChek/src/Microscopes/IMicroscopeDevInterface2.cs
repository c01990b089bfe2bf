using EVTARA.FIT.Devices;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Device interface of a microscope, as its discovery announces it.
    /// </summary>
    public interface IMicroscopeDevInterface2 : IDeviceInterface
    {
    }
}
