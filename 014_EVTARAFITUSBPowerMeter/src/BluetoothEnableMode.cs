namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Whether a PowerChek's Bluetooth module is on, and the mode byte sent with it.
    /// </summary>
    public class BluetoothEnableMode
    {
        public bool Enable { get; private set; }
        public byte Mode { get; private set; }

        public BluetoothEnableMode(bool enable, byte mode = 0)
        {
            this.Enable = enable;
            this.Mode = mode;
        }
    }
}
