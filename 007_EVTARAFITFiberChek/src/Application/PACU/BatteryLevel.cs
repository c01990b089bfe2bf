namespace EVTARA.FIT.FiberChek.Application.PACU
{
    /// <summary>
    /// Battery level in bars.
    /// </summary>
    public enum BatteryLevel
    {
        _0Bars = 0,
        _1Bars = 1,
        _2Bars = 2,
        _3Bars = 3,
        _4Bars = 4,
        _5Bars = 5
    }
}
