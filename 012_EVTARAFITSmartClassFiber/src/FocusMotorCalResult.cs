/*
 * Holds one focus motor calibration's exposure, minimum contrast, offset and integer result, and
 * formats all four into a single line of text.
 */
namespace EVTARA.FIT.SmartClassFiber
{
    public class FocusMotorCalResult
    {
        public double Exposure { get; set; }
        public double MinContrast { get; set; }
        public double Offset { get; set; }
        public int Result { get; set; }

        public override string ToString()
        {
            return string.Format("Focus Motor Calibration Result : Exposure {0} MinContrast {1} Offset {2} Result {3}", Exposure, MinContrast, Offset, Result);
        }
    }
}
