namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Class to encapsulate PowerChek product version.
    /// </summary>
    public class PowerChekProductInfo
    {
        public int ProductCode { get; set; }
        public int ProductNumber { get; set; }

        public PowerChekProductInfo(int code, int number)
        {
            this.ProductCode = code;
            this.ProductNumber = number;
        }
    }
}
