namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Units used for power measurements.
    /// </summary>
    public enum PowerUnits
    {
        dBm = 0,
        dB = 1,
        mW = 2
    }
}
