using System;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    /// <summary>
    /// Raised when a report has been written to disk: the file written and its format.
    /// </summary>
    public class WriteToDiskCompletedEventArgs : EventArgs
    {
        public WriteToDiskCompletedEventArgs(string filePath, ReportFormat format)
        {
            FilePath = filePath;
            Format = format;
        }

        public string FilePath { get; private set; }

        public ReportFormat Format { get; private set; }
    }
}
