/*
 * Plain mutable holder that pairs one wavelength with its limit and reference values. The
 * constructor copies its three arguments without any range checks.
 */
namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Class to encapsulate wavelength calibration values.
    /// </summary>
    public class WavelengthProperties
    {
        public int Wavelength { get; set; }
        public double Limit { get; set; }
        public double Reference { get; set; }

        public WavelengthProperties(int wave, double limit, double reference)
        {
            this.Wavelength = wave;
            this.Limit = limit;
            this.Reference = reference;
        }
    }
}
