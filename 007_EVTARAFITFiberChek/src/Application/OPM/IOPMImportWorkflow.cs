using System;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Import workflow interface specific to smart fiber devices; allows us to add
    /// capabilities common to ORCA/OPM for the workflows.
    /// </summary>
    public interface IOPMImportWorkflow
        : IImportWorkflow,
		  ILoadable
    {
	    IOPMDevice SelectedDevice { get; }

        bool IsStrataSyncEnabled { get; }
        void RunStrataSync(Action<SyncStatusEventArgs> syncStatusCallback);
        bool CanRunSSSync { get; }
        IStrataSyncDevice GetStrataSyncDevice();

        int StoredReadingCount { get; }
        ICATCommand DeleteStoredReadings { get; }
        event Action DeleteCompletedSuccessfully;
	}
}
