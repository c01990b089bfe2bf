using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
	/// <summary>
	/// Interface for an object that manages access to OPM devices.
	/// </summary>
	public interface IOPMDeviceManager :
		ISelector<IOPMDevice>
	{
		/// <summary>
		/// Gets the currently selection OPM.
		/// </summary>
		IOPMDevice SelectedOPM { get; }

		/// <summary>
		/// Gets a command that can be used to select an OPM device.
		/// </summary>
		ICATCommand<IOPMDevice> SetSelectedOPM { get; }

		/// <summary>
		/// Gets an observable collection of available OPM devices.
		/// </summary>
		System.Collections.ObjectModel.ReadOnlyObservableCollection<IOPMDevice> AvailableOPMs { get; }
        /// <summary>
        /// Gets or sets the reading log.
        /// </summary>
        IReadingsLogger ReadingsLogger { get; set; }
        /// <summary>
        /// Gets a command that can be used to start "setup" on the OPM
        /// device, where setup being wavelength/tip selection and battery
        /// status dialogs.
        /// </summary>
        ICATCommand<IOPMDevice> SetupDevice { get; }
	}
}
