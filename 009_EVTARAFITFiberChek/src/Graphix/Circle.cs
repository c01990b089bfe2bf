namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// A circle on an image overlay.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Circle
    {
        /// <summary>
        /// Creates a new instance of the <c>Circle</c>.
        /// </summary>
        public Circle()
        {
        }

        /// <summary>
        /// Creates a new instance of the <c>Circle</c>.
        /// </summary>
        public Circle(double x, double y, double r)
        {
            XCenter = x;
            YCenter = y;
            Radius = r;
        }

        /// <summary>
        /// Gets or sets the x center.
        /// </summary>
        public virtual double XCenter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the y center.
        /// </summary>
        public virtual double YCenter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the radius.
        /// </summary>
        public virtual double Radius
        {
            get;
            set;
        }
    }
}
