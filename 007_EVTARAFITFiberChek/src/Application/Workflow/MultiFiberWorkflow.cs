/*
 * Holds an inspection workflow manager reference that callers read and replace through
 * WorkflowManager.
 */
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
	public class MultiFiberWorkflow
	{
		#region Private Data Members

		private IInspectionWorkflowManager _workflowManager;

		#endregion

		#region Public Properties

		public void GoToLastSavedState()
		{
		}

		public IInspectionWorkflowManager WorkflowManager
		{
			get
			{
				return _workflowManager;
			}
			set
			{
				// The value is stored without checks, so null is accepted.
				_workflowManager = value;
			}
		}

		#endregion
	}
}
