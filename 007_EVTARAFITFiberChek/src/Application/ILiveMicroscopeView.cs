/*
 * Contract for a view given a video source and live microscope controls.
 */
namespace EVTARA.FIT.FiberChek.Application
{
    public interface ILiveMicroscopeView
    {
        IVideoSource VideoSource { get; set; }
        ILiveMicroscopeControls MicroscopeControls { get; set; }
    }
}
