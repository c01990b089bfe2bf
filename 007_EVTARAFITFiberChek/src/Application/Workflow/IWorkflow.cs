/*
 * Minimal workflow contract: a settable active flag, a read-only selected flag, and a reference to
 * its workflow manager.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface IWorkflow : INotifyPropertyChanged
    {
        bool IsActive { get; set; }
        bool IsSelected { get; }
        IWorkflowManager WorkflowManager { get; }
    }
}
