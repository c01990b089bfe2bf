namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Result of the LED normalization ("MFG" command): the shutter values found and the colour offset.
    /// </summary>
    public class LEDNormalizeResult
    {
        public int LowShutter { get; set; }
        public int HighShutter { get; set; }
        public double ColorOffest { get; set; }
        public bool Pass { get; set; }
    }
}
