using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// The battery status shown for a handset or adapter, from the charge state and health its device host reports.
    /// </summary>
    public static class BatteryStatusConverter
    {
        public static BatteryStatus? FromDevice(BatteryChargeState? chargeState, BatteryHealth? health)
        {
            if (health.HasValue && health != BatteryHealth.Good && health != BatteryHealth.Unknown)
            {
                return BatteryStatus.Error;
            }
            switch (chargeState)
            {
                case BatteryChargeState.Charging:
                    return BatteryStatus.Charging;
                case BatteryChargeState.Discharging:
                case BatteryChargeState.NotCharging:
                    return BatteryStatus.Discharging;
                case BatteryChargeState.Full:
                    return BatteryStatus.ChargeComplete;
                default:
                    return null;
            }
        }
    }
}
