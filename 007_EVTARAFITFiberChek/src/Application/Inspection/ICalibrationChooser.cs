using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Calibrations;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Interface for a <see cref="ILeftRightChooser<Calibration>"> that can have its 
	/// candidate/selected lists re-built.
	/// </summary>
	public interface ICalibrationChooser
		: ILeftRightChooser<Calibration>, 
          INotifyPropertyChanged
	{
		/// <summary>
		/// Re-builds the collections from a given set of calibrations.
		/// </summary>
		void RebuildCollections(IEnumerable<Calibration> calibrations);

		/// <summary>
		/// Applies indices and active flags for any calibrations currently in the choose 
		/// collections.
		/// </summary>
		void ApplyIndicesAndActiveFlags();
	}
}
