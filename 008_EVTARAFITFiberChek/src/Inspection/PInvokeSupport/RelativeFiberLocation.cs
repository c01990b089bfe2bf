/*
 * Extends FiberCircle with frame size, pan offsets and microns per pixel, from which the frame's
 * size in microns is derived. Both public constructors fill these fields through the protected
 * one.
 */
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    internal class RelativeFiberLocation : FiberCircle
    {
        /// <summary>
        /// Frame width in microns; for example, 640 pixels at 0.5 µm per pixel gives 320.
        /// </summary>
        public double WidthUM { get { return UMPerPixel * FrameWidth; } }
        public double HeightUM { get { return UMPerPixel * FrameHeight; } }
        protected RelativeFiberLocation( double centerX, double centerY, double radiusUM,
            double panX, double panY, int width, int height, double umPerPixel)
            : base( centerX, centerY, radiusUM )
        {
            FrameWidth = width;
            FrameHeight = height;
            PanX = panX;
            PanY = panY;
            UMPerPixel = umPerPixel;
        }

        public RelativeFiberLocation( MicroscopeFrameData viewport, double centerX, double centerY, double radiusUM )
            : this( centerX, centerY, radiusUM, viewport.PanX, viewport.PanY, viewport.Width, viewport.Height, viewport.Metadata.MicronsPerPixel )
        {
        }

        /// <summary>
        /// Rebuilds from another circle by dividing its center by the frame size and converting its
        /// pixel radius to microns with UMPerPixel.
        /// </summary>
        public RelativeFiberLocation( FiberCircle center )
            : this( center.XCenter/center.FrameWidth, center.YCenter/center.FrameHeight, center.Radius * center.UMPerPixel,
               center.PanX, center.PanY, center.FrameWidth, center.FrameHeight, center.UMPerPixel )
        {
        }

    }

}
