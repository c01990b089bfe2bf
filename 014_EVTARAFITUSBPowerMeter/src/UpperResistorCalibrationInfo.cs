namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// A calibration point of the meter's upper (high power) range: the reading measured.
    /// </summary>
    public class UpperResistorCalibrationInfo
    {
        public double Reading { get; private set; }

        public UpperResistorCalibrationInfo(double reading)
        {
            this.Reading = reading;
        }
    }
}
