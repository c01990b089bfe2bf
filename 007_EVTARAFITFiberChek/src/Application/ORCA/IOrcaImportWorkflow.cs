/*
 * Narrows the smart fiber import workflow to ORCA devices. It adds counts of new data, a switch to
 * import only new data, a file-conflict event and StrataSync members.
 */
using System;

using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.StrataSync;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Import workflow interface specific to ORCA devices.
    /// </summary>
    public interface IOrcaImportWorkflow
        : ISmartFiberImportWorkflow
    {
        /// <summary>
        /// Redeclares SelectedDevice with the ORCA type, hiding the IDataStorageDevice version from
        /// IImportWorkflow.
        /// </summary>
        IOrcaDevice SelectedDevice { get; }

        int NewInspectionReportCount { get; }
        int NewCapturedImageCount { get; }
        int NewGroupedReportCount { get; }
        int NewOPMReadingsCount { get; }

        bool ImportOnlyNewData { get; set; }

        event EventHandler<NameConflictEventArgs> ImportFileConflict;

        bool IsStrataSyncEnabled { get; }
        void RunStrataSync(Action<SyncStatusEventArgs> syncStatusCallback);
        bool CanRunSSSync { get; }
        IStrataSyncDevice GetStrataSyncDevice();
    }
}
