namespace EVTARA.FIT.FiberChek.Inspection.Reports
{    
    /// <summary>
    /// Status codes for the Consolidated secondary reports
    /// </summary>
    public enum ConsolidatedReportStatus
    {
        NotStarted,
        Started,
        PrimaryReportGenerating,
        PrimaryReportCompleted,
        SecondaryReportsGenerating,
        SecondaryReportsCompleted,
        Error,
    }
}
