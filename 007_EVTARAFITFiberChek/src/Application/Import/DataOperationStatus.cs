/*
 * Names the states of a data operation: not started, started, per-category phases, progress, and
 * the canceled or completed ends.
 */
using System;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    public enum DataOperationStatus
    {
        /// <summary>
        /// Values are implicit and start at 0, so reordering members renumbers every later one.
        /// </summary>
        NotStarted,
        Started,
        Reports,
        CapturedImages,
        OPMReadings,
        Progress,
        Canceled,
        CompletedSuccessfully,
        CompletedWithErrors
    }
}
