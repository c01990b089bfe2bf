using System;

using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Profiles;

using MicroscopeType = EVTARA.FIT.FiberChek.Microscopes.MicroscopeType;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// Intefrace for an objsect that provides a view model for a
    /// <see cref="InspectionProfile"/> setup tab that lets users
    /// create/edit/delete profiles.
    /// </summary>
    public interface IPCProfilesSetup
        : IProfilesSetupBase
    {
        /// <summary>
        /// Gets the microscope type selection for this
        /// profile setup tab.
        /// </summary>
        MicroscopeType SelectedMicroscopeType { get; }

        /// <summary>
        /// Gets the command that lets callers associate/disassociate
        /// microscopes and profiles.
        /// </summary>
        ICATCommand AssociateMicroscopes { get; }

        ICATCommand ImportProfiles { get; }
        ICATCommand ExportProfiles { get; }
        event EventHandler<NameConflictEventArgs> ImportProfileConflict;
        event EventHandler<NameConflictEventArgs> ExportProfileConflict;
    }
}
