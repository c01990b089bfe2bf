using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Fiber centre on the device's image ("CENTER x,y").
    /// </summary>
    public class FiberCenter
    {
        public FiberCenter()
        {
        }

        public FiberCenter(double xCenter, double yCenter)
        {
            XCenter = xCenter;
            YCenter = yCenter;
        }

        public double XCenter { get; set; }
        public double YCenter { get; set; }

        /// <summary>
        /// The centre as the device reads and writes it: "x,y".
        /// </summary>
        public override string ToString()
        {
            return XCenter.ToInvariantString() + "," + YCenter.ToInvariantString();
        }
    }
}
