namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Battery health reported by "BATTERY HEALTH" (the device's '/' and '_' are dropped before parsing).
    /// </summary>
    public enum BatteryHealth
    {
        Unknown = 0,
        Good,
        Overheat,
        Dead,
        OverVoltage,
        UnspecifiedFailure,
        Cold
    }
}
