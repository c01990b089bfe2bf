using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Application.Inspection;
namespace EVTARA.FIT.FiberChek.Application.Setup
{
	/// <summary>
	/// Interface for an objsect that provides a view model for a
	/// <see cref="InspectionProfile"/> setup tab that lets users
	/// create/edit/delete profiles.
	/// </summary>
	public interface IProfilesSetupBase
	{
		/// <summary>
		/// Gets a reference to a view model to use for editing the list of
		/// profiles.
		/// </summary>
		ILeftRightChooser<InspectionProfile> Chooser { get; }

		/// <summary>
		/// Gets the currently selected profile.
		/// </summary>
		InspectionProfile SelectedProfile { get; }

		#region Profile Commands
		ICATCommand NewProfile { get; }
		ICATCommand DuplicateProfile { get; }
		ICATCommand ViewProfile { get; }
		ICATCommand EditProfile { get; }
		ICATCommand DeleteProfile { get; }
		#endregion

		/// <summary>
		/// Gets a value indicating whether edits have been made to
		/// profiles during this session.
		/// </summary>
		bool HasEditedProfile { get; }
	}
}
