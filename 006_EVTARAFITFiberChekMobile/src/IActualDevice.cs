namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// A list entry standing for a device of the application's managers (SCFMicroscope, IOPMDevice, IOrcaDevice, IPacuDevice).
    /// </summary>
    public interface IActualDevice
    {
        object ActualDevice { get; }
    }
}
