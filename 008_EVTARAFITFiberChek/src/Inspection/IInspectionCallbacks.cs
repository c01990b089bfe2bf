using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Inspection
{
	public interface IInspectionCallbacks
	{
		/// <summary>
		/// Event notified when the inspection events starts.
		/// Note: Completion indicates that the images are captured and being
		/// analysed.
		/// </summary>
		void InspectionStarted();

		/// <summary>
		/// Event notified when the inspection capture process completes.
		/// (Note this is not a complete inspection, but just captur,e analysis
		/// may be still running)
		/// </summary>
		void InspectionCaptureCompleted();

		/// <summary>
		/// Event notified when the inspection event completes.
		/// </summary>
		void InspectionCompleted(FCProDocumentVisuals document, CombinedInspectionResult result);
	}
}
