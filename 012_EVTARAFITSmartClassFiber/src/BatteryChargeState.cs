namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Charge state reported by "BATTERY CHARGESTATE" (the device's '/' is dropped before parsing).
    /// </summary>
    public enum BatteryChargeState
    {
        Unknown = 0,
        Charging,
        Discharging,
        NotCharging,
        Full
    }
}
