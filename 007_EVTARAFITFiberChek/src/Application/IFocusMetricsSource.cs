/*
 * Contract for a focus measurement source: an event for new focus metrics, plus the current focus
 * quality, its maximum and the focus region.
 */
using System;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IFocusMetricsSource
    {
        event EventHandler<FocusMetricsEventArgs> NewFocusMetrics;

        double CurrentFocusQuality { get; }
        double CurrentFocusQualityMax { get; }
        FocusRegion CurrentFocusRegion { get; }
    }
}
