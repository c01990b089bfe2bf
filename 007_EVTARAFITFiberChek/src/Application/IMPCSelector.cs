/*
 * Contract for a selector that extends microscope selection to inspection profiles, calibrations
 * and connector definitions, and is an ISelector for microscopes, calibrations and profiles. Each
 * of the three adds the same trio of members: the selected item, a command to set it and a
 * read-only observable list of available items. Connectors get the trio but no ISelector
 * interface.
 */
using System.Collections.ObjectModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IMPCSelector : IMicroscopeSelector, ISelector<MicroscopeBase>, ISelector<FiberChek.Calibrations.Calibration>, ISelector<FiberChek.Profiles.InspectionProfile>
    {
        FiberChek.Profiles.InspectionProfile SelectedProfile { get; }
        ICATCommand<FiberChek.Profiles.InspectionProfile> SetSelectedProfile { get; }
        ReadOnlyObservableCollection<FiberChek.Profiles.InspectionProfile> AvailableProfiles { get; }

        FiberChek.Calibrations.Calibration SelectedCalibration { get; }
        ICATCommand<FiberChek.Calibrations.Calibration> SetSelectedCalibration { get; }
        ReadOnlyObservableCollection<FiberChek.Calibrations.Calibration> AvailableCalibrations { get; }

        IConnectorDefinition SelectedConnector { get; }
        ICATCommand<IConnectorDefinition> SetSelectedConnector { get; }
        ReadOnlyObservableCollection<IConnectorDefinition> AvailableConnectors { get; }
    }
}
