using System.Collections.Generic;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The calibration values stored on the meter, as pairs of numbers: first those of the resistors, then those of the wavelengths.
    /// </summary>
    public class CalibrationValues
    {
        public IList<double> ResistorValues { get; private set; }
        public IList<double> WavelengthValues { get; private set; }

        public CalibrationValues()
        {
            this.ResistorValues = new List<double>();
            this.WavelengthValues = new List<double>();
        }
    }
}
