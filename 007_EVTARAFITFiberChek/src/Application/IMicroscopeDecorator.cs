/*
 * Combines video source, live controls and focus metrics for one MicroscopeBase, with a separate
 * event for that microscope's property changes.
 */
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IMicroscopeDecorator : IVideoSource, ILiveMicroscopeControls, IFocusMetricsSource
    {
        MicroscopeBase Microscope { get; }

        event PropertyChangedEventHandler MicroscopePropertyChanged;
    }
}
