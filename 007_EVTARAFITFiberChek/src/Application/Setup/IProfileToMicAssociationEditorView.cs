using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	/// <summary>
	/// Defines the view interface for a user interface that edits
	/// profile-to-microscope assignments.
	/// </summary>
	public interface IProfileToMicAssociationEditorView
	{
		/// <summary>
		/// Shows the editor user interface, editing the given list.
		/// </summary>
		bool Show(IList<ScopeAssociation> associations);
	}
}
