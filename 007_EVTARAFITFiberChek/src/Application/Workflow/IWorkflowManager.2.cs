namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// The manager a workflow belongs to; <see cref="IWorkflowManager{T}"/> lists its workflows.
    /// </summary>
    public interface IWorkflowManager
    {
    }
}
