namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Bluetooth status of a PowerChek device.
    /// </summary>
    public enum PowerChekBluetoothStatus
    {
        OFF = 0,
        ON,
        CONNECTED
    }
}
