/*
 * Extends a selector of OPM devices with the selected OPM, a command that changes it, and a
 * read-only observable list of available OPMs.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Application.OPM;

namespace EVTARA.FIT.FiberChek.Application.Mocks
{
	public interface IOPMDeviceManager
		: ISelector<IOPMDevice>
	{
		IOPMDevice SelectedOPM { get; }

		ICATCommand<IOPMDevice> SetSelectedOPM { get; }

		System.Collections.ObjectModel.ReadOnlyObservableCollection<IOPMDevice> AvailableOPMs { get; }
	}
}
