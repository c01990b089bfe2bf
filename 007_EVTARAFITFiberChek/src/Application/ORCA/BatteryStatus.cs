namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Battery state reported by a device.
    /// </summary>
    public enum BatteryStatus
    {
        Charging = 0,
        Discharging = 1,
        ChargeComplete = 2,
        NoBattery = 3,
        Error = 4
    }
}
