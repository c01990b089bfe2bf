namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Time after which the handset switches off or starts its screen saver ("TIMEOUT" command).
    /// </summary>
    public enum AutoOffTime
    {
        Never = 0,
        OneMin,
        FiveMin,
        TenMin,
        ThirtyMin
    }
}
