using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    /// <summary>
    /// Tracks the fiber's hole across frames: the centre found in a frame (as the device reports it in the frame's
    /// metadata), kept as an absolute, normalised place on the sensor so that frames at other zoom and pan find it again.
    /// A high-magnification frame shows half the sensor, its top left corner at the frame's pan.
    /// </summary>
    public class FiberCenter
    {
        private readonly int _width, _height;
        private readonly double _scale;
        private FiberCircle _absolute;

        public FiberCenter(int width, int height, double scale, int maxImagePixels, bool usePInvokeHoleFinder)
        {
            _width = width;
            _height = height;
            _scale = scale;
            UsePInvokeHoleFinder = usePInvokeHoleFinder;
        }

        public bool UsePInvokeHoleFinder { get; private set; }

        public bool Known()
        {
            return _absolute != null;
        }

        /// <summary>The hole in the frame, its radius from the profile's cladding when the frame has none; null when not found.</summary>
        public FiberCircle Find(MicroscopeFrameData frame, InspectionProfile profile)
        {
            FiberCircle found = frame.Metadata.FiberCircle;
            if (found == null || found.XCenter <= 0 || found.YCenter <= 0 || found.XCenter >= frame.Width || found.YCenter >= frame.Height)
                return null;

            double radius = found.Radius;
            if (radius < 0 && profile != null && frame.Metadata.MicronsPerPixel > 0)
                radius = 0.5 * profile.CladdingDiameter / frame.Metadata.MicronsPerPixel;
            var circle = new FiberCircle(found.XCenter, found.YCenter, radius * _scale, frame.Width, frame.Height);
            circle.PanX = frame.PanX;
            circle.PanY = frame.PanY;
            circle.UMPerPixel = frame.Metadata.MicronsPerPixel;
            return circle;
        }

        /// <summary>Finds the hole and keeps it; a frame without one forgets it.</summary>
        public FiberCircle Track(MicroscopeFrameData frame, InspectionProfile profile)
        {
            FiberCircle circle = Find(frame, profile);
            _absolute = circle != null ? GetAbsoluteLocation(circle) : null;
            return circle;
        }

        /// <summary>The kept hole in the given frame's pixels.</summary>
        public FiberCircle Last(MicroscopeFrameData frame)
        {
            if (_absolute == null)
                return null;
            bool zoomed = frame.PanX != 0 || frame.PanY != 0;
            double zoom = zoomed ? 2.0 : 1.0;
            var circle = new FiberCircle((_absolute.XCenter - frame.PanX) * zoom * frame.Width,
                (_absolute.YCenter - frame.PanY) * zoom * frame.Height, _absolute.Radius * zoom * frame.Width, frame.Width, frame.Height);
            circle.PanX = frame.PanX;
            circle.PanY = frame.PanY;
            return circle;
        }

        /// <summary>The circle as a normalised place on the whole sensor (0..1).</summary>
        public FiberCircle GetAbsoluteLocation(FiberCircle circle)
        {
            double w = circle.FrameWidth > 0 ? circle.FrameWidth : _width;
            double h = circle.FrameHeight > 0 ? circle.FrameHeight : _height;
            bool zoomed = circle.PanX != 0 || circle.PanY != 0;
            double zoom = zoomed ? 0.5 : 1.0;
            return new FiberCircle(circle.PanX + circle.XCenter / w * zoom, circle.PanY + circle.YCenter / h * zoom, circle.Radius / w * zoom);
        }
    }
}
