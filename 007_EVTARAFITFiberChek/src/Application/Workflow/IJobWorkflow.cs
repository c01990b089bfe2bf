using System;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface IJobWorkflow : ITestWorkflow
    {
        /// <summary>
        /// Set to true when the job is started (either for a new job or a restart).
        /// </summary>
        bool IsStarted { get; }

        string JobName { get; }
        string DataDirectory { get; }
        ITestLabelProvider LabelProvider { get; }
        JobInfo JobInfo { get; }

        /// <summary>
        /// Starts a new job.
        /// </summary>
        /// <param name="jobInfo"></param>
        /// <param name="labelProvider"></param>
        void StartJob(JobInfo jobInfo, ITestLabelProvider labelProvider, int startIndex);

        void StartJob(JobInfo jobInfo, ITestLabelProvider labelProvider, int startIndex, IUserInfo userInfo);

        ICATCommand<int> GoToFiberIndex { get; }
        bool CanGoToFiberIndex(int index);
        ICATCommand<int> ClearInspectionResult { get; }

        ICATCommand RejectFiber { get; }
        ICATCommand NextFiber { get; }
        ICATCommand ViewCurrentInspection { get; }

        int CurrentFiberIndex { get; }
        int TestedFiberCount { get; }
        CombinedInspectionResult CurrentInspectionResult { get; }

        bool? CurrentTestResult { get; }
        string CurrentTestName { get; }
        string CurrentTestComments { get; set; }

        ICATCommand DiscardJob { get; }
        ICATCommand SaveAndCloseJob { get; }

        bool IsStartingOver { get; }
        event EventHandler StartedOver;

        /// <summary>
        /// Updated the overall progress of the consolidated report as each fiber is inspected. 
        /// Fiber numbers/count, and the current image being etc is provided.
        /// </summary>
        event EventHandler<ConsolidatedReportEventArgs> ReportProgressUpdated;

    }
}
