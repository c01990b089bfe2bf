/*
 * Contract for choosing a microscope: the selected one, a command to set it, a read-only
 * observable list to choose from, a setup command and a parameterised command that selects the
 * next available microscope.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IMicroscopeSelector : ISelector<MicroscopeBase>, INotifyPropertyChanged
    {
        MicroscopeBase SelectedMicroscope { get; }
        ICATCommand<MicroscopeBase> SetSelectedMicroscope { get; }
        ReadOnlyObservableCollection<MicroscopeBase> AvailableMicroscopes { get; }
        ICATCommand<MicroscopeBase> SetupMicroscope { get; }
        IParameterizedCATCommand<bool> SelectNextAvailableMicroscope { get; }
    }
}
