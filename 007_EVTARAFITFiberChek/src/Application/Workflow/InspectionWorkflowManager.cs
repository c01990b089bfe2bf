/*
 * Holds a fixed, read-only list with the quick-test workflow. It sets the workflow's manager
 * back-reference and makes it the selected workflow. Nothing changes after construction, so
 * PropertyChanged is never raised here.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// The microscope view's workflows: the quick test, which is selected.
    /// </summary>
    public class InspectionWorkflowManager : IInspectionWorkflowManager
    {
        public InspectionWorkflowManager(QuickTestWorkflow quickTestWorkflow)
        {
            quickTestWorkflow.WorkflowManager = this;
            AvailableWorkflows = new ReadOnlyObservableCollection<IInspectionWorkflow>(new ObservableCollection<IInspectionWorkflow> { quickTestWorkflow });
            SelectedWorkflow = quickTestWorkflow;
            // Flagging it selected makes the workflow re-check its video, which starts only if it
            // is also active and live.
            quickTestWorkflow.IsSelected = true;
        }

        public ReadOnlyObservableCollection<IInspectionWorkflow> AvailableWorkflows { get; private set; }

        public IInspectionWorkflow SelectedWorkflow { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
