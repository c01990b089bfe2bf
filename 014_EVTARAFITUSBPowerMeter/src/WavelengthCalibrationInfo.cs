namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// A calibration point of one wavelength: the reading measured at it, and the device's reply report.
    /// </summary>
    public class WavelengthCalibrationInfo
    {
        public int Wavelength { get; private set; }
        public double Value { get; private set; }
        public byte[] HIDResponse { get; set; }

        public WavelengthCalibrationInfo(int wavelength, double value)
        {
            this.Wavelength = wavelength;
            this.Value = value;
        }
    }
}
