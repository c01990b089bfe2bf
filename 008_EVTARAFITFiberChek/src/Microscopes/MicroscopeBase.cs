namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Base of the microscope models (SCFMicroscope). The reports name the microscope they were made with by this type;
    /// the members the microscope model shares come with SCFMicroscope.
    /// </summary>
    public abstract class MicroscopeBase
    {
    }
}
