using System;


using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;


namespace EVTARA.FIT.FiberChek.Application.Import
{
    /// <summary>
    /// Interface for workflows that support the import of test data.
    /// </summary>
    public interface IImportWorkflow
          : IWorkflow,
          System.ComponentModel.INotifyPropertyChanged,
		  ILoadable
    {
        /// <summary>
        /// Gets the device type associated with this workflow; may be used
        /// to extract out a "common" workflow.
        /// </summary>
        Type SpecificDeviceTypeKey { get; }
        /// <summary>
        /// Gets an observable collection of available data storage devices.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyObservableCollection<IDataStorageDevice> AvailableDevices { get; }
        /// <summary>
        /// Command to set the selected device.
        /// </summary>
        ICATCommand<IDataStorageDevice> SetSelectedDevice { get; }
        /// <summary>
        /// Gets the selected data storage device.
        /// </summary>
        IDataStorageDevice SelectedDevice { get; }
        /// <summary>
        /// Gets the workflow manager for this workflow; the workflow manager
        /// supports a collection of workflows that are related.
        /// </summary>
        IImportWorkflowManager WorkflowManager { get; }
        /// <summary>
        /// Gets/sets the import destination folder path.
        /// </summary>
        string ImportDestinationPath { get; set; }
        /// <summary>
        /// Starts the import.
        /// </summary>
        ICATCommand Import { get; }

        /// <summary>
        /// Forces a refresh; called by the workflow manager in response to
        /// "activate"
        /// </summary>
        void Refresh();

        /// <summary>
        /// Returns a value indicating whether a refresh is needed.
        /// </summary>
        bool NeedsRefresh { get; }

        event Action ImportCompletedSuccessfully;
    }

    /// <summary>
    /// Inteface for managing the execution of import workflows.
    /// </summary>
    public interface IImportWorkflowManager
        : IWorkflowManager<IImportWorkflow>
    {
        System.Collections.ObjectModel.ReadOnlyObservableCollection<IDataStorageDevice>
            AvailableDevices { get; }

        ICATCommand<IDataStorageDevice> SetSelectedDevice { get; }

        IDataStorageDevice SelectedDevice { get; }

        void AddWorkflow(IImportWorkflow workflow);
    }
}
