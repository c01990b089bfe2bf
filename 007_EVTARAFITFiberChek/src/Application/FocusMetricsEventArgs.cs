using System;

using EVTARA.FIT.FiberChek.Microscopes;


namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Event arguments for an event that passes along focus quality metrics.
    /// </summary>
    public class FocusMetricsEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="focus">Current focus score</param>
        /// <param name="focusHW">Current focus score halfwidth</param>       
        /// <param name="region">Focus region in which focus score was based on</param>
        public FocusMetricsEventArgs(double focus, double focusHW, FocusRegion region)
        {
            CurrentFocusQuality = focus;
            CurrentFocusQualityMax = focusHW;
            CurrentFocusRegion = region;
        }

        /// <summary>
        /// Current focus quality
        /// </summary>
        public double CurrentFocusQuality
        {
            get;
            private set;
        }

        /// <summary>
        /// Current focus quality maximum; that is, maximum value 'CurrentFocusQuality' can be
        /// </summary>
        public double CurrentFocusQualityMax
        {
            get;
            private set;
        }

        /// <summary>
        /// Focus region based on last algorithm run
        /// </summary>
        public FocusRegion CurrentFocusRegion
        {
            get;
            private set;
        }
    }
}
