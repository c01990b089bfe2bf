namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Logical device mode of an ORCA device.
    /// </summary>
    public enum OrcaLogicalDevice
    {
        NONE = 0,
        OPM = 1,
        PCM = 2
    }
}
