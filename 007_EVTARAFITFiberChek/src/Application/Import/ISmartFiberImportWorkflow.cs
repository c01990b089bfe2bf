using System;
using System.Linq;
using System.ComponentModel;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.Logging;


namespace EVTARA.FIT.FiberChek.Application.Import
{
        /// <summary>
    /// Interface for a workflow that supports exporting data from a "smart fiber" device,
    /// i.e. ORCA or OPM.  This workflow takes inspection report, image, OPM reading,
    /// and other information stored on a physical or logical device and exports it or
    /// imports it into the FiberChek Pro database.
    /// </summary>
    /// <seealso cref="IImportWorkflow" />
    public interface ISmartFiberImportWorkflow
        : IImportWorkflow,
          INotifyPropertyChanged,
		  ILoadable
    {
        /// <summary>
        /// Gets a count of the report that will be imported/exported
        /// with the next export.
        /// </summary>
        int InspectionReportCount { get; }

        /// <summary>
        /// Gets a count of the grouped reports that will be imported/exported
        /// with the next export.
        /// </summary>
        int GroupedInspectionReportCount { get; }
        /// <summary>
        /// Returns a count of the captured images that will be imported/exported
        /// with the next export.
        /// </summary>
        int CapturedImageCount { get; }
        /// <summary>
        /// Returns a count of the OPM readings that will be exported.
        /// </summary>
        int OPMReadingsCount { get; }

        /// <summary>
        /// Event that gets raised with status as the import progresses.
        /// </summary>
        event EventHandler<ImportEventArgs> ImportStatusUpdated;
        /// <summary>
        /// Cancels an ongoing export.
        /// </summary>
        void CancelImport();

        ICATCommand DeleteAllStoredData { get; }

        event EventHandler<ImportEventArgs> DeleteStatusUpdated;
        void CancelDeleteAllStoredData();

        /// <summary>
        /// Event that occurs as StrataSync data is uploaded.
        /// </summary>
        event EventHandler<SyncStatusEventArgs> SSStatusUpdated;
    }
}
