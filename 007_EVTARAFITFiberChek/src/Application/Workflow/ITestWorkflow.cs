/*
 * Adds inspection to the capture workflow. It adds flags for frozen, inspected and archived states
 * and a command that tests the fiber. Events mark when an inspection starts, when its image
 * capture ends, and when it completes with the combined result. Further members view and save
 * reports, raise archive events, and open a saved file.
 */
using System;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Application.Inspection;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface ITestWorkflow : ICaptureWorkflow
    {
        bool IsFrozen { get; }
        bool IsInspected { get; }
        bool IsArchived { get; }

        CombinedInspectionResult LastInspectionResult { get; }
        IInspectionDocumentModel InspectionDocumentModel { get; }

        ICATCommand TestFiber { get; }

        IEvent InspectionStartedEvent { get; }
        IEvent InspectionImageCaptureCompletedEvent { get; }
        /// <summary>
        /// Delivers the combined result to subscribers once inspection is done.
        /// </summary>
        IEvent<CombinedInspectionResult> InspectionCompletedEvent { get; }

        ICATCommand ViewReportDetails { get; }
        ICATCommand ViewReport { get; }
        /// <summary>
        /// Takes two string parameters for saving a report.
        /// </summary>
        IParameterizedCATCommand<String, String> SaveReport { get; }
        IEvent ReportArchiveStartedEvent { get; }
        /// <summary>
        /// Carries a string with the archive event, while the start event carries none.
        /// </summary>
        IEvent<string> ReportArchivedEvent { get; }

        void OpenFile(string filePath);
        bool IsOpenedFileState { get; }
    }
}
