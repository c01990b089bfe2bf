/*
 * CalibrationEditor has no fields and no base class, and its constructor and Close action do
 * nothing, so it can be created or closed in any order without setup.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public class CalibrationEditor
	{
		public CalibrationEditor ()
		{
		}

		#region Exposed Actions

		public void Close ()
		{
		}

		#endregion
	}
}
