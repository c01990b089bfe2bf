using System;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Properties;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Common;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Services.Update;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    public enum DataOperationStatus
    {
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
