namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Marks an object that a discovery can announce as arrived or removed.
    /// </summary>
    public interface IDiscoverable
    {
    }
}
