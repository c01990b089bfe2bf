using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// The inspection workflows (the quick test among them) and the one selected for the microscope view.
    /// </summary>
    public interface IInspectionWorkflowManager : IWorkflowManager<IInspectionWorkflow>, INotifyPropertyChanged
    {
    }
}
