/*
 * Typed view of a workflow manager over workflows of type T.
 */
using EVTARA.FIT.Applications.Events;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// T must be an IWorkflow. The list of available workflows is read-only and observable, and one
    /// of type T is exposed as selected.
    /// </summary>
    public interface IWorkflowManager<T>:IWorkflowManager where T:IWorkflow
    {
        ReadOnlyObservableCollection<T> AvailableWorkflows { get; }
        T SelectedWorkflow { get; }
    }
}
