/*
 * Quick-test inspection workflow. It inherits IInspectionWorkflow directly, not ITestWorkflow, yet
 * it redeclares the same live, capture, test, report and open-file members, and adds a Mode that
 * can be set. State flags show whether the view is live, frozen, inspected or archived. Events
 * mark capture, inspection, archiving and report progress, and the results of the last capture and
 * inspection stay available.
 */
using System;
using EVTARA.FIT.Applications.Commanding;
using System.ComponentModel;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Application.Inspection;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// Chooses what the quick test does: run a test, or freeze the image.
    /// </summary>
    public enum QuickTestMode
    {
        Test,
        Freeze
    }

    public interface IQuickTestWorkflow : IInspectionWorkflow, INotifyPropertyChanged
    {
        bool IsLive { get; }
        bool IsFrozen { get; }
        bool IsInspected { get; }
        bool IsArchived { get; }
        /// <summary>
        /// Settable, unlike the state flags above, which can only be read.
        /// </summary>
        QuickTestMode Mode { get; set; }
        
        /// <summary>
        /// Offered here as a measurement, beside the combined inspection result exposed further
        /// down.
        /// </summary>
        IEndfaceMeasurement CurrentResult { get; }
        IEndfaceDocumentModel EndfaceDocumentModel { get; }

        ICATCommand GoLive { get; }
        ICATCommand Capture { get; }
        ICATCommand<string> SaveImage { get; }
        
        ICATCommand TestFiber { get; }

        /// <summary>
        /// A command that takes two string parameters.
        /// </summary>
        IParameterizedCATCommand<String, String> SaveReport { get; }
        ICATCommand ViewReport { get; }
        ICATCommand ViewReportDetails { get; }

        IEvent GoLiveEvent { get; }
        IEvent<FCProImage> ImageCapturedEvent { get; }

        IEvent InspectionStartedEvent { get; }
        IEvent InspectionImageCaptureCompletedEvent { get; }
        /// <summary>
        /// Carries the combined inspection result when an inspection finishes.
        /// </summary>
        IEvent<CombinedInspectionResult> InspectionCompletedEvent { get; }

        IEvent ReportArchiveStartedEvent { get; }
        /// <summary>
        /// Carries a string when a report has been archived.
        /// </summary>
        IEvent<string> ReportArchivedEvent { get; }

        /// <summary>
        /// Opening a file is tracked by IsOpenedFileState, which follows.
        /// </summary>
        void OpenFile(string filePath);
        bool IsOpenedFileState { get; }

        /// <summary>
        /// Updated the overall progress of the consolidated report as each fiber is inspected. 
        /// Fiber numbers/count, and the current image being etc is provided.
        /// </summary>
        event EventHandler<ConsolidatedReportEventArgs> ReportProgressUpdated;

        /// <summary>
        /// Together with the next property, holds the latest image and inspection result.
        /// </summary>
        FCProImage LastCapturedImage { get; }
        CombinedInspectionResult LastInspectionResult { get; }

        IInspectionDocumentModel InspectionDocumentModel { get; }

    }
}
