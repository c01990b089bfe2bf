namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Interface for creating/editing calibrations.
	/// </summary>
	public interface ICalibrationEditorView
	{
		/// <summary>
		/// Shows a dialog associated with the given editor view model.
		/// </summary>
		bool Show(CalibrationEditor editor);
	}
}
