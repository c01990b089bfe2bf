/*
 * Contract for a view combining a video source, a captured-image event, live controls and a
 * settable IsLive flag.
 */
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IMicroscopeView
    {
        IVideoSource VideoSource { get; set; }
        IEvent<FCProImage> ImageCapturedEvent { get; set; }
        ILiveMicroscopeControls MicroscopeControls { get; set; }

        bool IsLive { get; set; }

    }
}
