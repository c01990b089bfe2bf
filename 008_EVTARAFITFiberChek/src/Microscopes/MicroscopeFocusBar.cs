using System;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// The focus bar of a microscope: the last focus value, the best seen since the settings last changed,
    /// and the region (red, yellow, green) a focus value falls in.
    /// </summary>
    public class MicroscopeFocusBar : IFocusBar
    {
        private FocusValue _last;
        private double _yellow, _green;

        public OPTICAL_SYSTEM Optics { get; set; }

        public double HighWaterMark { get; private set; }

        public FocusValue Last()
        {
            return _last;
        }

        public void Add(FocusValue value)
        {
            if (value != null)
            {
                _last = value;
                HighWaterMark = Math.Max(HighWaterMark, value.Focus);
            }
        }

        /// <summary>
        /// Takes the calibration's focus limits (none: relative to the best focus seen) and starts a new high-water mark.
        /// </summary>
        public void Update(Calibration cal, bool isHighMag, bool adapterLiveFrame)
        {
            _yellow = cal != null ? cal.MinRawFocus : 0;
            _green = cal != null ? cal.NominalRawFocus : 0;
            HighWaterMark = 0;
        }

        /// <summary>
        /// Region of a focus value (0..1) against the device's thresholds (0..255).
        /// </summary>
        public FocusRegion GetFocusRegion(double focusValue, int greenThreshold, int yellowThreshold)
        {
            double value = focusValue * 255.0;
            if (value < 0)
                return FocusRegion.NULL;
            return value >= greenThreshold ? FocusRegion.GREEN : (value >= yellowThreshold ? FocusRegion.YELLOW : FocusRegion.RED);
        }

        public FocusRegion GetFocusRegion(double focusValue)
        {
            double green = _green > 0 ? _green : 0.9 * HighWaterMark;
            double yellow = _yellow > 0 ? _yellow : 0.7 * HighWaterMark;
            if (green <= 0)
                return FocusRegion.NONE;
            return focusValue >= green ? FocusRegion.GREEN : (focusValue >= yellow ? FocusRegion.YELLOW : FocusRegion.RED);
        }

        /// <summary>
        /// Sharpness of an 8-bit frame (mean step between neighbouring pixels, 0..1), over the fiber when it is known.
        /// </summary>
        public double Measure(MicroscopeFrameData frame, FiberCircle circle)
        {
            int x0 = 0, y0 = 0, x1 = frame.Width - 1, y1 = frame.Height;
            if (circle != null && circle.Radius > 0)
            {
                x0 = Math.Max(0, (int)(circle.XCenter - circle.Radius));
                x1 = Math.Min(frame.Width - 1, (int)(circle.XCenter + circle.Radius));
                y0 = Math.Max(0, (int)(circle.YCenter - circle.Radius));
                y1 = Math.Min(frame.Height, (int)(circle.YCenter + circle.Radius));
            }
            long sum = 0, count = 0;
            for (int y = y0; y < y1; y++)
            {
                int row = y * frame.Stride;
                for (int x = x0; x < x1; x++, count++)
                    sum += Math.Abs(frame.ImageBytes[row + x + 1] - frame.ImageBytes[row + x]);
            }
            return count == 0 ? 0 : sum / (255.0 * count);
        }
    }
}
