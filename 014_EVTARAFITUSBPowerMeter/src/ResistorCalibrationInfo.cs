namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// A calibration point of one of the meter's eight transimpedance resistors: the reading measured through it,
    /// and the device's reply report.
    /// </summary>
    public class ResistorCalibrationInfo
    {
        public int Resistor { get; private set; }
        public double Value { get; private set; }
        public byte[] HIDResponse { get; set; }

        public ResistorCalibrationInfo(int resistor, double value)
        {
            this.Resistor = resistor;
            this.Value = value;
        }
    }
}
