using System;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Calibrations;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Interface for objects that provide a view model for the calibrations
	/// setup tab.
	/// </summary>
	public interface ICalibrationsSetup
	{
		/// <summary>
		/// Gets a reference to a view model to use for editing the list of
		/// calibrations.
		/// </summary>
		ILeftRightChooser<Calibration> Chooser { get; }
		/// <summary>
		/// Gets the currently selected calibration.
		/// </summary>
		Calibration SelectedCalibration { get; }

		ICATCommand NewCalibration { get; }
        ICATCommand DuplicateCalibration { get; }
		ICATCommand EditCalibration { get; }
		ICATCommand DeleteCalibration { get; }
        ICATCommand AddPasswordProtection { get; }
        ICATCommand RemovePasswordProtection { get; }

		/// <summary>
		/// Gets a value indicating whether changes were made to calibrations during this editing
		/// session.
		/// </summary>
		bool MadeCalibrationEdits { get; }
		/// <summary>
		/// Gets the maximum number of active calibrations allowed.
		/// </summary>
		int MaxNumActiveCalibrations { get; }

        ICATCommand ExportCalibrations { get; }
        ICATCommand ImportCalibrations { get; }
        event EventHandler<NameConflictEventArgs> ImportCalibrationConflict;
	}
}
