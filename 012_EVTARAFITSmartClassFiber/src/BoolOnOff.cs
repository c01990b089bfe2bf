namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// A switch as the device's commands write it.
    /// </summary>
    public enum BoolOnOff
    {
        OFF = 0,
        ON
    }
}
