namespace EVTARA.FIT.FiberChek.Application.Setup
{
	/// <summary>
	/// Interface for an object that displays the user interface
	/// for a profile editor.
	/// </summary>
	public interface IProfileEditorView
	{
		/// <summary>
		/// Shows a user interface that displays/edits the profile
		/// associated with the given view model.
		/// </summary>
		bool Show(ProfileEditor editorModel);
	}
}
