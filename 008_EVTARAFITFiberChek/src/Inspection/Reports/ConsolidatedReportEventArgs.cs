using System;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    /// <summary>
    /// Progress of a consolidated (multi fiber) report: its status, the count of parts done out of the target count,
    /// and the file the status is about.
    /// </summary>
    public class ConsolidatedReportEventArgs : EventArgs
    {
        public ConsolidatedReportEventArgs(ConsolidatedReportStatus status, int currentCount, int targetCount, string filePath, ReportFormat format)
        {
            Status = status;
            CurrentCount = currentCount;
            TargetCount = targetCount;
            FilePath = filePath;
            Format = format;
        }

        public ConsolidatedReportStatus Status { get; private set; }

        public int CurrentCount { get; private set; }

        public int TargetCount { get; private set; }

        public string FilePath { get; private set; }

        public ReportFormat Format { get; private set; }
    }
}
